namespace play_car.vo.user_data;
